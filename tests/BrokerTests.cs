/*
 * Checks that the connector builds its proxies and stubs through brokers that the caller supplies,
 * and that a malformed request ends only its own connection. Each test registers a server with its
 * own NamingBrokers and unregisters it in Dispose.
 */
using System;

using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Chconfigi.Tests
{
    public class BrokerTests : IDisposable
    {
        readonly RecordingConfiguration mServer = new RecordingConfiguration();
        readonly NamingBrokers mServerBrokers = new NamingBrokers();
        readonly NamingBrokers mClientBrokers = new NamingBrokers();

        public BrokerTests()
        {
            ContradictionConfigurationConnector.RegisterServerUsingBrokers(mServer, mServerBrokers);
        }

        public void Dispose()
        {
            ContradictionConfigurationConnector.UnregisterServer();
        }

        [Fact]
        public void DerivedBrokersMakeTheProxiesAndStubs()
        {
            var client = ContradictionConfigurationConnector.ConnectUsingBrokers(mClientBrokers);
            client.OpenBuilder().Commit();
            ContradictionConfigurationConnector.Disconnect(client);

            // The root configuration stub is made on connect and the builder stub only when
            // OpenBuilder runs; the client makes its proxies in the same order.
            Assert.Equal(new[] { "MakeContradictionConfigurationStub", "MakeBuilderStub" }, ((NamingBroker)mServerBrokers.Chconfigi).Made);
            Assert.Equal(new[] { "MakeContradictionConfigurationProxy", "MakeBuilderProxy" }, ((NamingBroker)mClientBrokers.Chconfigi).Made);
            Assert.Single(mServer.Builder.Calls);
        }

        [Fact]
        public void UnknownFunctionClosesOnlyThatConnection()
        {
            var client = ContradictionConfigurationConnector.ConnectUsingBrokers(mClientBrokers);
            var ch = ((NamingBroker)mClientBrokers.Chconfigi).Connection;
            // Hand-built request of 4 + 1 + 4 = 9 bytes: stub id 0, a zero byte, then a builder
            // function id.
            var request = ch.Allocate(sizeof(int) + sizeof(byte) + sizeof(int));
            IntMarshaller.Encode(request.Writer, 0, ch);
            ByteMarshaller.Encode(request.Writer, 0, ch);
            IntMarshaller.Encode(request.Writer, (int)FunctionID.BUILDER_COMMIT, ch);

            // Null means that the server closed the connection instead of replying, so the
            // client's proxy on it fails as well.
            Assert.Null(ch.Send(request, true));
            Assert.ThrowsAny<Exception>(() => client.OpenBuilder());

            // A new connection still works, and the single recorded call shows that the hand-built
            // request never reached the builder.
            var second = ContradictionConfigurationConnector.Connect();
            second.OpenBuilder().Commit();
            ContradictionConfigurationConnector.Disconnect(second);
            Assert.Single(mServer.Builder.Calls);
        }
    }
}
