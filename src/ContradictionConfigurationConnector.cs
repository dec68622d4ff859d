/*
 * Static entry point for the CHCONFIGI service. On the server side it registers an
 * IContradictionConfiguration under the service name with a stub factory. On the client side it
 * connects, sends the connect function to the root stub, and gets back a proxy plus the server's
 * version string. All overloads go through one Connector held in sInstance and fill in defaults:
 * remote access off and a new InterfaceBrokers.
 */
using System;

using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi
{
    public class ContradictionConfigurationConnector : Connector
    {
        const String CLIENT_VERSION = "1.0.0";
        /// <summary>
        /// Shared by every static method, so registration, connection and disconnection all use the
        /// same Connector state.
        /// </summary>
        static ContradictionConfigurationConnector sInstance = new ContradictionConfigurationConnector();

        public static void RegisterServer(IContradictionConfiguration instance)
        {
            RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
        }

        public static void RegisterServer(IContradictionConfiguration instance, bool allowRemote)
        {
            RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
        }

        public static void RegisterServerUsingBrokers(IContradictionConfiguration instance, IInterfaceBrokers brokers)
        {
            RegisterServerUsingBrokers(instance, false, brokers);
        }

        public static void RegisterServerUsingBrokers(IContradictionConfiguration instance, bool allowRemote, IInterfaceBrokers brokers)
        {
            // Set on every registration, ahead of RegisterServerImpl.
            sInstance.SetProtocolChksum("935323411383438CDF1B9673A730601A");
            // The factory builds the root stub for the given instance through the brokers. The
            // list names the module chconfigi, the same name passed to GetModuleId by the proxies
            // and stubs.
            sInstance.RegisterServerImpl("CHCONFIGI", allowRemote, typeof(IContradictionConfiguration), instance, (key, id, ch) => brokers.Chconfigi.MakeContradictionConfigurationStub(key, id, ch, brokers, instance), new System.Collections.Generic.List<System.String>{"chconfigi"});
        }

        public static void UnregisterServer()
        {
            sInstance.UnregisterServerImpl();
        }

        public static IContradictionConfiguration Connect()
        {
            return ConnectUsingBrokers(null, new InterfaceBrokers());
        }

        public static IContradictionConfiguration Connect(string host)
        {
            return ConnectUsingBrokers(host, new InterfaceBrokers());
        }

        public static IContradictionConfiguration ConnectUsingBrokers(IInterfaceBrokers brokers)
        {
            return ConnectUsingBrokers(null, brokers);
        }

        public static IContradictionConfiguration ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
        {
            // host is null when one of the overloads without a host is used. The module list
            // matches the one used at registration.
            var ch = sInstance.ConnectImpl("CHCONFIGI", host, new System.Collections.Generic.List<System.String>{"chconfigi"});
            // The following call and arguments will be sent to the backend that implements the connect function of the service.
            var toBackend = ch.Allocate(sizeof(System.Int32) + sizeof(byte) + sizeof(System.Int32));
            // Stub id 0 and module 0 address the service's root stub, which handles the connect
            // function.
            IntMarshaller.Encode(toBackend.Writer, 0, ch);
            ByteMarshaller.Encode(toBackend.Writer, 0, ch);
            IntMarshaller.Encode(toBackend.Writer, (Int32)FunctionID.CONTRADICTIONCONFIGURATION__CONNECT, ch);
            // Send pauses the current thread until the response has been received. It returns the response in a byte stream.
            var receiveFromBackend = ch.Send(toBackend, true);
            // This stream is used for decoding the return value.
			var ret = ContradictionConfigurationMarshaller.Decode(receiveFromBackend.Reader, ch, brokers);
            // Decode order must match the stub's CONNECT reply: the configuration's stub id first,
            // then the version string.
            var serverVersion = StringMarshaller.Decode(receiveFromBackend.Reader, ch);
            ch.Free(receiveFromBackend);
            // A version mismatch only triggers the assertion; the proxy decoded above is still
            // returned.
            Dus.Assert(serverVersion == CLIENT_VERSION, "Server version differs from client version (" + serverVersion + " != " + CLIENT_VERSION + ")");
            return ret;
        }

        public static void Disconnect(IContradictionConfiguration connectorProxy)
        {
            // Works only on a value returned by Connect, because it must be a
            // ContradictionConfigurationProxy to reach its connection handler.
            sInstance.DisconnectImpl((connectorProxy as ContradictionConfigurationProxy).GetConnectionHandler());
        }
    }
}
