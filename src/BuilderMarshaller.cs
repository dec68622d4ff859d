/*
 * Carries IBuilder calls across a connection: BuilderMarshaller writes a builder as a single Int32
 * stub id, BuilderProxy on the client turns each IBuilder call into a request and sends it, and
 * BuilderStub on the server decodes that request and calls the real builder. Each request begins
 * with the stub id, the module byte and an Int32 FunctionID, followed by the arguments in
 * parameter order, and the stub must read them back in exactly that order. Proxy and stub each
 * keep a reference count that starts at 1. When released, the proxy sends its whole count in one
 * remove-ref request, and the stub lowers its count by that amount through the connection handler.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi
{
    public static class BuilderMarshaller
    {
        /// <summary>
        /// The size does not depend on the value, because only a stub id is ever written, so a null
        /// builder still reports one Int32.
        /// </summary>
        public static int SizeOf(IBuilder value)
        {
            return sizeof(Int32);
        }

        public static void Encode(BinaryWriter toSend, IBuilder builder, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // On a client the builder handed in must already be a proxy, and its own StubId is
            // written, so the server sees the id of its own stub. On the server the handler is
            // asked for a stub keyed on the builder, with a factory that lets the broker build a
            // BuilderStub when one is needed, and that stub's id is written.
            if (!ch.IsServer)
            {
                // Don't make a proxy for a proxy
                var proxy = builder as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(builder, typeof(IBuilder), (key,id,handler) => brokers.Chconfigi.MakeBuilderStub(key, id, handler, brokers, builder));
                toSend.Write(stub.Id);
            }
        }

        /// <summary>
        /// Mirrors Encode by reading the Int32 stub id. On a client it obtains a proxy for that id
        /// through the broker factory. On the server it looks up the stub and returns the real
        /// builder it wraps, so server code gets its own object back rather than a proxy.
        /// </summary>
        public static IBuilder Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IBuilder ret = null;

            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // Client
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Chconfigi.MakeBuilderProxy(id, handler, brokers)) as IBuilder;
            }
            else
            {
                // Server
                var stub = ch.GetStub(stubId);
                ret = brokers.Chconfigi.GetBuilderInstance(stub);
            }

            return ret;
        }
    }

    /// <summary>
    /// Client-side IBuilder whose methods each build a request from a 9-byte header (Int32 stub id,
    /// byte module id, Int32 function id) plus the encoded arguments. Each method sends the request
    /// and waits for the reply, which carries no data for these void methods and is freed at once.
    /// </summary>
    class BuilderProxy : IBuilder, IProxy
    {
        /// <summary>
        /// Set by ReleaseReferences so the finalizer does not release a second time.
        /// </summary>
        bool mDisposed;
        public int StubId { get; }
        ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 for the reference this proxy was created with, and IncreaseReferenceCount
        /// adds one per further hand-out. ReleaseReferences sends the total so the stub can drop
        /// them all at once; for example, a count of 3 sends amount 3.
        /// </summary>
        private int mReferenceCount = 1;
        private byte mModuleId;

        internal BuilderProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            // The module id is resolved once here and written into every request.
            mModuleId = mConnectionHandler.GetModuleId("chconfigi");
        }

        ~BuilderProxy()
        {
            // Fallback for when ReleaseReferences was never called. Exceptions are swallowed
            // because one escaping a finalizer would end the process.
            try
            {
                if (!mDisposed)
                    ReleaseReferences();
            }
            catch (Exception) { }
        }

        public void ReleaseReferences()
        {
            // Marked disposed first, so a finalizer running later skips the release.
            mDisposed = true;

            // With no live connection nothing is sent, but the proxy is still removed from the
            // handler below.
            if (mConnectionHandler.IsConnected)
            {
                // Header plus one Int32: 4 + 1 + 4 + 4 = 13 bytes, the last Int32 being the
                // reference count to drop.
                var toBackend = mConnectionHandler.Allocate(sizeof(Int32) + sizeof(byte) + sizeof(Int32) + sizeof(Int32));
                IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.BUILDER__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(toBackend.Writer, mReferenceCount, mConnectionHandler);
                var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
                mConnectionHandler.Free(receiveFromBackend);
            }

            // Runs whether or not the request was sent, so the handler no longer holds this proxy
            // under the stub id.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Locked because hand-outs may come from several threads.
            lock (this)
            {
                mReferenceCount++;
            }
        }

        public void CreateNumericAttribute(String name, Range values)
        {
            // The request size is the 9-byte header plus each argument's own SizeOf. It is
            // computed before Allocate so the buffer fits what the encoders below write.
            var requestSize = sizeof(Int32) + sizeof(byte) + sizeof(Int32);
            requestSize += StringMarshaller.SizeOf(name);
            requestSize += RangeMarshaller.SizeOf(values);
            var toBackend = mConnectionHandler.Allocate(requestSize);
            IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.BUILDER_CREATE_NUMERIC_ATTRIBUTE, mConnectionHandler);
            StringMarshaller.Encode(toBackend.Writer, name, mConnectionHandler);
            // Arguments are encoded in the order BuilderStub decodes them: name, then range.
            RangeMarshaller.Encode(toBackend.Writer, values, mConnectionHandler, mBrokers);
            // Send blocks until the reply arrives. The reply carries no data and is only freed.
            var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
            mConnectionHandler.Free(receiveFromBackend);

            // Keeps the proxy reachable until the reply is back, so the finalizer cannot release
            // the remote reference while the call is still running.
            GC.KeepAlive(this);
        }

        public void CreateSymbolicAttribute(String name, List<string> values)
        {
            var requestSize = sizeof(Int32) + sizeof(byte) + sizeof(Int32);
            requestSize += StringMarshaller.SizeOf(name);
            requestSize += SymbolListMarshaller.SizeOf(values);
            var toBackend = mConnectionHandler.Allocate(requestSize);
            IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.BUILDER_CREATE_SYMBOLIC_ATTRIBUTE, mConnectionHandler);
            StringMarshaller.Encode(toBackend.Writer, name, mConnectionHandler);
            SymbolListMarshaller.Encode(toBackend.Writer, values, mConnectionHandler, mBrokers);
            var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
            mConnectionHandler.Free(receiveFromBackend);

            GC.KeepAlive(this);
        }

        public void SetSymbolAvailability(String name, List<string> values, Boolean availability)
        {
            var requestSize = sizeof(Int32) + sizeof(byte) + sizeof(Int32);
            requestSize += StringMarshaller.SizeOf(name);
            requestSize += SymbolListMarshaller.SizeOf(values);
            // Same pattern with a third argument. The bool must follow the symbol list to match
            // the stub's decode order.
            requestSize += BoolMarshaller.SizeOf(availability);
            var toBackend = mConnectionHandler.Allocate(requestSize);
            IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.BUILDER_SET_SYMBOL_AVAILABILITY, mConnectionHandler);
            StringMarshaller.Encode(toBackend.Writer, name, mConnectionHandler);
            SymbolListMarshaller.Encode(toBackend.Writer, values, mConnectionHandler, mBrokers);
            BoolMarshaller.Encode(toBackend.Writer, availability, mConnectionHandler);
            var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
            mConnectionHandler.Free(receiveFromBackend);

            GC.KeepAlive(this);
        }

        public void AddContradiction(List<Predicate> predicates, ContradictionType type, String label, String description)
        {
            var requestSize = sizeof(Int32) + sizeof(byte) + sizeof(Int32);
            requestSize += PredicateListMarshaller.SizeOf(predicates);
            requestSize += ContradictionTypeMarshaller.SizeOf(type);
            requestSize += StringMarshaller.SizeOf(label);
            requestSize += StringMarshaller.SizeOf(description);
            var toBackend = mConnectionHandler.Allocate(requestSize);
            IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.BUILDER_ADD_CONTRADICTION, mConnectionHandler);
            // Wire order is predicates, type, label, description, matching the stub's
            // ADD_CONTRADICTION case.
            PredicateListMarshaller.Encode(toBackend.Writer, predicates, mConnectionHandler, mBrokers);
            ContradictionTypeMarshaller.Encode(toBackend.Writer, type, mConnectionHandler);
            StringMarshaller.Encode(toBackend.Writer, label, mConnectionHandler);
            StringMarshaller.Encode(toBackend.Writer, description, mConnectionHandler);
            var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
            mConnectionHandler.Free(receiveFromBackend);

            GC.KeepAlive(this);
        }

        public void Commit()
        {
            // Commit has no arguments, so the request is only the 9-byte header.
            var requestSize = sizeof(Int32) + sizeof(byte) + sizeof(Int32);
            var toBackend = mConnectionHandler.Allocate(requestSize);
            IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.BUILDER_COMMIT, mConnectionHandler);
            var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
            mConnectionHandler.Free(receiveFromBackend);

            GC.KeepAlive(this);

        }
    }

    /// <summary>
    /// Server-side counterpart of BuilderProxy: holds the real builder, decodes each request, calls
    /// the builder and answers with an empty response.
    /// </summary>
    class BuilderStub : IStub
    {
        /// <summary>
        /// The real builder that calls are forwarded to. The broker's GetBuilderInstance reads it
        /// when Decode on the server resolves a stub id.
        /// </summary>
        internal IBuilder Instance { get; }

        private readonly byte mModuleId;
        public int Id { get; }
        public object Key { get; }
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;


        /// <summary>
        /// Count of client references, starting at 1. It is changed through the connection handler.
        /// </summary>
        private int mReferenceCount = 1;

        internal BuilderStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IBuilder instance)
        {
            mModuleId = ch.GetModuleId("chconfigi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        /// <summary>
        /// Returns true for every method id.
        /// </summary>
        public Boolean LogCall(Int32 methodId)
        {
            return true;
        }

        /// <summary>
        /// Expects the reader to be positioned past the stub id, at the module byte. The module
        /// byte is read so the function id after it can be reached.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            var toClient = default(ByteStream);
            var moduleId = ByteMarshaller.Decode(data.Reader, ch);
            var functionId = IntMarshaller.Decode(data.Reader, ch);
            switch ((FunctionID)functionId)
            {
                // Drops as many references as the proxy reported. The change goes through the
                // connection handler rather than directly.
                case FunctionID.BUILDER__REMOVE_REF:
                    {
                        var amount = IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);
                        toClient = ch.Allocate(0);
                        ch.Free(data);
                        break;
                    }
                case FunctionID.BUILDER_CREATE_NUMERIC_ATTRIBUTE:
                    {
                        var name = StringMarshaller.Decode(data.Reader, ch);
                        var values = RangeMarshaller.Decode(data.Reader, ch, mBrokers);
                        // The request buffer is freed only after every argument has been decoded
                        // from it, and before the builder is called.
                        ch.Free(data);
                        Instance.CreateNumericAttribute(name, values);
                        // Void methods reply with an empty response, which still tells the blocked
                        // proxy that the call finished.
                        const int responseSize = 0;
                        toClient = ch.Allocate(responseSize);
                        break;
                    }
                case FunctionID.BUILDER_CREATE_SYMBOLIC_ATTRIBUTE:
                    {
                        var name = StringMarshaller.Decode(data.Reader, ch);
                        var values = SymbolListMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);
                        Instance.CreateSymbolicAttribute(name, values);
                        const int responseSize = 0;
                        toClient = ch.Allocate(responseSize);
                        break;
                    }
                case FunctionID.BUILDER_SET_SYMBOL_AVAILABILITY:
                    {
                        var name = StringMarshaller.Decode(data.Reader, ch);
                        var values = SymbolListMarshaller.Decode(data.Reader, ch, mBrokers);
                        var availability = BoolMarshaller.Decode(data.Reader, ch);
                        ch.Free(data);
                        Instance.SetSymbolAvailability(name, values, availability);
                        const int responseSize = 0;
                        toClient = ch.Allocate(responseSize);
                        break;
                    }
                case FunctionID.BUILDER_ADD_CONTRADICTION:
                    {
                        var predicates = PredicateListMarshaller.Decode(data.Reader, ch, mBrokers);
                        var type = ContradictionTypeMarshaller.Decode(data.Reader, ch);
                        var label = StringMarshaller.Decode(data.Reader, ch);
                        var description = StringMarshaller.Decode(data.Reader, ch);
                        ch.Free(data);
                        Instance.AddContradiction(predicates, type, label, description);
                        const int responseSize = 0;
                        toClient = ch.Allocate(responseSize);
                        break;
                    }
                case FunctionID.BUILDER_COMMIT:
                    {
                        ch.Free(data);
                        Instance.Commit();
                        const int responseSize = 0;
                        toClient = ch.Allocate(responseSize);
                        break;
                    }
                // Any function id not handled above is reported through Dus.Fatal together with
                // its number.
                default:                
                    {
                        Dus.Fatal("Unsupported method: " + functionId);
                        break;
                    }
            }

            return toClient;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        /// <summary>
        /// Subtracts amount and returns what is left; for example, 3 minus 3 gives 0. The assertion
        /// catches a release of more references than were counted.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        /// <summary>
        /// Passes the stub and its interface type to the connection handler instead of changing the
        /// count here.
        /// </summary>
        void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IBuilder));
        }

    }
}
