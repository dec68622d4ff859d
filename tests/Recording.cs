/*
 * Server-side doubles and brokers for the tests. RecordingConfiguration hands out one
 * RecordingBuilder, which stores every call as its method name and an argument array for the tests
 * to inspect afterwards. NamingBroker forwards each factory call to InterfaceBroker after noting
 * its name, and it keeps the connection on which the client's configuration proxy was made, so
 * that a test can send raw requests over it. NamingBrokers exposes one such broker as Chconfigi.
 */
using System.Collections.Generic;

using Ixvera.Proglibs.Ipc2;

// The connector is one static per process, so tests that register a server run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Chconfigi.Tests
{
    /// <summary>
    /// The caller's builder on the server side: records each call with its arguments.
    /// </summary>
    class RecordingBuilder : IBuilder
    {
        /// <summary>
        /// Arguments are kept as the objects received, so the tests cast them back, for example to
        /// Range or List&lt;Predicate&gt;.
        /// </summary>
        public readonly List<(string Method, object[] Args)> Calls = new List<(string Method, object[] Args)>();

        public void CreateNumericAttribute(string name, Range values)
        {
            Calls.Add((nameof(CreateNumericAttribute), new object[] { name, values }));
        }

        public void CreateSymbolicAttribute(string name, List<string> values)
        {
            Calls.Add((nameof(CreateSymbolicAttribute), new object[] { name, values }));
        }

        public void SetSymbolAvailability(string name, List<string> values, bool availability)
        {
            Calls.Add((nameof(SetSymbolAvailability), new object[] { name, values, availability }));
        }

        public void AddContradiction(List<Predicate> predicates, ContradictionType type, string label, string description)
        {
            Calls.Add((nameof(AddContradiction), new object[] { predicates, type, label, description }));
        }

        public void Commit()
        {
            Calls.Add((nameof(Commit), new object[0]));
        }
    }

    class RecordingConfiguration : IContradictionConfiguration
    {
        /// <summary>
        /// Every OpenBuilder returns this one builder, so all the calls in a test, whatever proxy
        /// sent them, land in one list.
        /// </summary>
        public readonly RecordingBuilder Builder = new RecordingBuilder();

        public IBuilder OpenBuilder()
        {
            return Builder;
        }
    }

    /// <summary>
    /// A derived broker: names each factory it is asked for, and keeps the client's connection.
    /// </summary>
    class NamingBroker : InterfaceBroker
    {
        /// <summary>
        /// Names in the order the factories were asked for; BrokerTests compares this sequence
        /// exactly.
        /// </summary>
        public readonly List<string> Made = new List<string>();
        public ConnectionHandler Connection;

        public override IProxy MakeBuilderProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Made.Add(nameof(MakeBuilderProxy));
            return base.MakeBuilderProxy(id, ch, brokers);
        }

        public override IStub MakeBuilderStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IBuilder instance)
        {
            Made.Add(nameof(MakeBuilderStub));
            return base.MakeBuilderStub(key, id, ch, brokers, instance);
        }

        public override IProxy MakeContradictionConfigurationProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Made.Add(nameof(MakeContradictionConfigurationProxy));
            // Only the configuration proxy factory sets this, so it stays null on a broker that
            // never makes that proxy, such as the server's.
            Connection = ch;
            return base.MakeContradictionConfigurationProxy(id, ch, brokers);
        }

        public override IStub MakeContradictionConfigurationStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IContradictionConfiguration instance)
        {
            Made.Add(nameof(MakeContradictionConfigurationStub));
            return base.MakeContradictionConfigurationStub(key, id, ch, brokers, instance);
        }
    }

    class NamingBrokers : IInterfaceBrokers
    {
        /// <summary>
        /// Each NamingBrokers owns a separate broker, so the server and the client record into
        /// different Made lists.
        /// </summary>
        public InterfaceBroker Chconfigi { get; } = new NamingBroker();
    }
}
