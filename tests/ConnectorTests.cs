/*
 * Drives the builder across a real loopback connection and checks what the server-side
 * RecordingBuilder got. The tests cover each call with its arguments in order, the three predicate
 * kinds kept apart, proxy reuse, the release of stubs and a call refused on the client. The
 * constructor registers a server and connects before each test; Dispose disconnects and
 * unregisters after it.
 */
using System;
using System.Collections.Generic;

using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Chconfigi.Tests
{
    /// <summary>
    /// Each test registers a server, connects to it over loopback and drives its builder.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        readonly RecordingConfiguration mServer = new RecordingConfiguration();
        readonly IContradictionConfiguration mClient;

        public ConnectorTests()
        {
            ContradictionConfigurationConnector.RegisterServer(mServer);
            mClient = ContradictionConfigurationConnector.Connect();
        }

        public void Dispose()
        {
            // The first test already disconnects and unregisters, so it relies on both calls
            // tolerating a second run.
            ContradictionConfigurationConnector.Disconnect(mClient);
            ContradictionConfigurationConnector.UnregisterServer();
        }

        static Range MakeRange(int lower, int upper)
        {
            return new Range { LowerBound = lower, UpperBound = upper };
        }

        [Fact]
        public void ConnectGivesAProxyAndFailsWithoutAServer()
        {
            Assert.IsAssignableFrom<IProxy>(mClient);
            ContradictionConfigurationConnector.Disconnect(mClient);
            ContradictionConfigurationConnector.UnregisterServer();

            // With no server registered, Connect is expected to throw rather than give back a dead
            // proxy.
            Assert.ThrowsAny<Exception>(() => ContradictionConfigurationConnector.Connect());
        }

        [Fact]
        public void CreateNumericAttributeArrives()
        {
            mClient.OpenBuilder().CreateNumericAttribute("width", MakeRange(1, 10));

            var call = Assert.Single(mServer.Builder.Calls);
            Assert.Equal(nameof(IBuilder.CreateNumericAttribute), call.Method);
            Assert.Equal("width", call.Args[0]);
            // The range arrives as a Range object carrying both bounds, 1 and 10.
            var range = (Range)call.Args[1];
            Assert.Equal(1, range.LowerBound);
            Assert.Equal(10, range.UpperBound);
        }

        [Fact]
        public void OpenBuilderTwiceGivesTheSameProxy()
        {
            // Expects the second OpenBuilder to hand back the very proxy of the first, not an
            // equal copy.
            Assert.Same(mClient.OpenBuilder(), mClient.OpenBuilder());
        }

        [Fact]
        public void CreateSymbolicAttributeArrivesInOrder()
        {
            mClient.OpenBuilder().CreateSymbolicAttribute("colour", new List<string> { "red", "green", "blue" });

            var call = Assert.Single(mServer.Builder.Calls);
            Assert.Equal(nameof(IBuilder.CreateSymbolicAttribute), call.Method);
            Assert.Equal("colour", call.Args[0]);
            // The symbols keep their order across the connection: red, green, blue.
            Assert.Equal(new List<string> { "red", "green", "blue" }, call.Args[1]);
        }

        [Fact]
        public void SetSymbolAvailabilityArrivesWithItsFlag()
        {
            var builder = mClient.OpenBuilder();
            builder.SetSymbolAvailability("colour", new List<string> { "red", "blue" }, true);
            builder.SetSymbolAvailability("size", new List<string> { "large" }, false);

            // Two calls on one builder are recorded in the order sent, each with its own flag,
            // true and then false.
            Assert.Equal(2, mServer.Builder.Calls.Count);
            Assert.Equal(new object[] { "colour", new List<string> { "red", "blue" }, true }, mServer.Builder.Calls[0].Args);
            Assert.Equal(new object[] { "size", new List<string> { "large" }, false }, mServer.Builder.Calls[1].Args);
        }

        [Fact]
        public void AddContradictionArrivesWithEachPredicateKind()
        {
            var numeric = new NumericPredicate { Name = "width", IncludedValues = new List<Range> { MakeRange(1, 2), MakeRange(5, 9) } };
            var symbolic = new SymbolicPredicate { Name = "colour", IncludedValues = new List<string> { "red", "blue" } };
            var plain = new Predicate { Name = "express" };

            mClient.OpenBuilder().AddContradiction(new List<Predicate> { numeric, symbolic, plain }, ContradictionType.NotSupported, "label", "description");

            var call = Assert.Single(mServer.Builder.Calls);
            var predicates = (List<Predicate>)call.Args[0];
            Assert.Equal(3, predicates.Count);
            // IsType checks the exact type, so a numeric or symbolic predicate that arrives as a
            // plain Predicate, or the reverse, fails here; Equals then compares name and values.
            Assert.True(numeric.Equals(Assert.IsType<NumericPredicate>(predicates[0])));
            Assert.True(symbolic.Equals(Assert.IsType<SymbolicPredicate>(predicates[1])));
            Assert.True(plain.Equals(Assert.IsType<Predicate>(predicates[2])));
            // Args[1..] skips the predicate list, leaving the type, label and description.
            Assert.Equal(new object[] { ContradictionType.NotSupported, "label", "description" }, call.Args[1..]);
        }

        [Fact]
        public void CommitArrives()
        {
            mClient.OpenBuilder().Commit();

            Assert.Equal(nameof(IBuilder.Commit), Assert.Single(mServer.Builder.Calls).Method);
        }

        [Fact]
        public void ReleasingEveryReferenceDropsTheStub()
        {
            var builder = (IProxy)mClient.OpenBuilder();
            // Both calls give one proxy, so ReleaseReferences has to drop every reference it
            // holds. The reopened builder then has a new stub id, which shows that the old stub
            // was gone, and it still works.
            Assert.Same(builder, mClient.OpenBuilder());
            builder.ReleaseReferences();

            var reopened = (IProxy)mClient.OpenBuilder();
            Assert.NotEqual(builder.StubId, reopened.StubId);
            ((IBuilder)reopened).Commit();
            Assert.Single(mServer.Builder.Calls);
        }

        [Fact]
        public void NumericPredicateWithoutValuesFailsOnTheClient()
        {
            var builder = mClient.OpenBuilder();
            var broken = new NumericPredicate { Name = "width", IncludedValues = null };

            // A null value list makes the call throw on the client. The Commit that follows is the
            // only recorded call, so nothing of the failed call reached the server and the
            // connection still works.
            Assert.ThrowsAny<Exception>(() => builder.AddContradiction(new List<Predicate> { broken }, ContradictionType.Violation, "label", "description"));
            builder.Commit();

            Assert.Equal(nameof(IBuilder.Commit), Assert.Single(mServer.Builder.Calls).Method);
        }
    }
}
