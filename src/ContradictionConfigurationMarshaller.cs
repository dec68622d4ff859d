/*
 * Carries IContradictionConfiguration across a connection the same way builders are carried. The
 * marshaller writes the object as an Int32 stub id, ContradictionConfigurationProxy sends requests
 * from the client, and ContradictionConfigurationStub decodes them on the server and calls the
 * real object. The stub also answers the connect function by returning its instance and the server
 * version. OpenBuilder returns a builder that reaches the client as a BuilderProxy through
 * BuilderMarshaller.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi
{
    public static class ContradictionConfigurationMarshaller
    {
        /// <summary>
        /// Always one Int32, whatever the value, because only a stub id goes on the wire.
        /// </summary>
        public static int SizeOf(IContradictionConfiguration value)
        {
            return sizeof(Int32);
        }

        public static void Encode(BinaryWriter toSend, IContradictionConfiguration contradictionConfiguration, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // On a client the value must be a proxy, and its own StubId is written. On the server
            // a stub is obtained for the real object, keyed on that object, and its id is written.
            if (!ch.IsServer)
            {
                // Don't make a proxy for a proxy
                var proxy = contradictionConfiguration as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(contradictionConfiguration, typeof(IContradictionConfiguration), (key,id,handler) => brokers.Chconfigi.MakeContradictionConfigurationStub(key, id, handler, brokers, contradictionConfiguration));
                toSend.Write(stub.Id);
            }
        }

        /// <summary>
        /// On a client the id becomes a proxy created through the broker. On the server it resolves
        /// back to the real object held by the stub.
        /// </summary>
        public static IContradictionConfiguration Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IContradictionConfiguration ret = null;

            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // Client
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Chconfigi.MakeContradictionConfigurationProxy(id, handler, brokers)) as IContradictionConfiguration;
            }
            else
            {
                // Server
                var stub = ch.GetStub(stubId);
                ret = brokers.Chconfigi.GetContradictionConfigurationInstance(stub);
            }

            return ret;
        }
    }

    class ContradictionConfigurationProxy : IContradictionConfiguration, IProxy
    {
        bool mDisposed;
        public int StubId { get; }
        ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 and is sent whole in the remove-ref request, so one request releases every
        /// reference this proxy holds.
        /// </summary>
        private int mReferenceCount = 1;
        private byte mModuleId;

        internal ContradictionConfigurationProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("chconfigi");
        }

        ~ContradictionConfigurationProxy()
        {
            // Finalizer fallback. Exceptions are swallowed because one escaping a finalizer would
            // end the process.
            try
            {
                if (!mDisposed)
                    ReleaseReferences();
            }
            catch (Exception) { }
        }

        public void ReleaseReferences()
        {
            // Set first, so a later finalizer run does not release again.
            mDisposed = true;

            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: the 9-byte header plus the Int32 reference count.
                var toBackend = mConnectionHandler.Allocate(sizeof(Int32) + sizeof(byte) + sizeof(Int32) + sizeof(Int32));
                IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.CONTRADICTIONCONFIGURATION__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(toBackend.Writer, mReferenceCount, mConnectionHandler);
                var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
                mConnectionHandler.Free(receiveFromBackend);
            }

            // Runs even when disconnected and no request was sent.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                mReferenceCount++;
            }
        }

        /// <summary>
        /// Used by the connector's Disconnect to reach the connection this proxy was created on.
        /// </summary>
        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }

        public IBuilder OpenBuilder()
        {
            // OpenBuilder takes no arguments, so the request is the 9-byte header only.
            var requestSize = sizeof(Int32) + sizeof(byte) + sizeof(Int32);
            var toBackend = mConnectionHandler.Allocate(requestSize);
            IntMarshaller.Encode(toBackend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toBackend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.CONTRADICTIONCONFIGURATION_OPEN_BUILDER, mConnectionHandler);
            var receiveFromBackend = mConnectionHandler.Send(toBackend, true);
            // A null reply means the connection dropped during the call, leaving no return value
            // to decode.
            Dus.Assert(receiveFromBackend != null, "The connection was lost unexpectedly during method call but 'ContradictionConfiguration.OpenBuilder' has a return value or out params!");
            // The reply holds the builder's stub id, which Decode turns into a BuilderProxy on
            // this connection.
            var ret = BuilderMarshaller.Decode(receiveFromBackend.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(receiveFromBackend);

            // Keeps the proxy alive until the reply is read, so its finalizer cannot release the
            // remote reference mid-call.
            GC.KeepAlive(this);

            return ret;
        }
    }

    class ContradictionConfigurationStub : IStub
    {
        internal IContradictionConfiguration Instance { get; }

        private readonly byte mModuleId;
        public int Id { get; }
        public object Key { get; }
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Sent to the client in the connect reply, where the connector compares it with its own
        /// version.
        /// </summary>
        private const String SERVER_VERSION = "1.0.0";

        private int mReferenceCount = 1;

        internal ContradictionConfigurationStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IContradictionConfiguration instance)
        {
            mModuleId = ch.GetModuleId("chconfigi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        public Boolean LogCall(Int32 methodId)
        {
            return true;
        }

        /// <summary>
        /// The reader starts at the module byte, so the stub id ahead of it must already have been
        /// read.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            var toClient = default(ByteStream);
            var moduleId = ByteMarshaller.Decode(data.Reader, ch);
            var functionId = IntMarshaller.Decode(data.Reader, ch);
            switch ((FunctionID)functionId)
            {
                case FunctionID.CONTRADICTIONCONFIGURATION__CONNECT:
                    {
                        // The reply is this stub's instance encoded as a stub id, followed by the
                        // version string. Its size is summed from both before allocating.
                        var responseSize = 0;
                        responseSize += ContradictionConfigurationMarshaller.SizeOf(this.Instance);
                        responseSize += StringMarshaller.SizeOf(SERVER_VERSION);

                        toClient = ch.Allocate(responseSize);
                        ch.Free(data);
                        // On the server Encode obtains a stub for Instance, so the client ends up
                        // with a proxy for the registered object.
                        ContradictionConfigurationMarshaller.Encode(toClient.Writer, Instance, ch, mBrokers);
                        StringMarshaller.Encode(toClient.Writer, SERVER_VERSION, ch);
                        break;
                    }
                case FunctionID.CONTRADICTIONCONFIGURATION__REMOVE_REF:
                    {
                        var amount = IntMarshaller.Decode(data.Reader, ch);
                        // Releases the amount sent by the proxy through the connection handler.
                        DecreaseReferenceCountLocked(amount);
                        toClient = ch.Allocate(0);
                        ch.Free(data);
                        break;
                    }
                case FunctionID.CONTRADICTIONCONFIGURATION_OPEN_BUILDER:
                    {
                        // There are no arguments to read, so the request is freed before the call.
                        ch.Free(data);
                        var retBuilder = Instance.OpenBuilder();
                        var responseSize = 0;
                        responseSize += BuilderMarshaller.SizeOf(retBuilder);
                        toClient = ch.Allocate(responseSize);
                        // Encoding the returned builder on the server obtains a BuilderStub for it
                        // and writes only that stub's id.
                        BuilderMarshaller.Encode(toClient.Writer, retBuilder, ch, mBrokers);
                        break;
                    }
                // Unknown function ids are reported through Dus.Fatal.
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
        /// Returns the remaining count; for example, 1 minus 1 gives 0. The assertion fires if it
        /// drops below zero.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IContradictionConfiguration));
        }

    }
}
