/*
 * Supplies the factories that the marshallers and connector use to create proxies and stubs, and
 * to get the real object back from a stub. The methods are virtual, so a subclass passed in as the
 * brokers can substitute its own proxy or stub types. InterfaceBrokers exposes one InterfaceBroker
 * as Chconfigi.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi
{
    public class InterfaceBroker
    {
        // Interface Builder

        public virtual IProxy MakeBuilderProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new BuilderProxy(id, ch, brokers);
        }

        public virtual IStub MakeBuilderStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IBuilder instance)
        {
            return new BuilderStub(key, id, ch, brokers, instance);
        }

        public virtual IBuilder GetBuilderInstance(IStub stub)
        {
            // Expects a BuilderStub, the type MakeBuilderStub creates, and returns the builder it
            // wraps.
            return (stub as BuilderStub).Instance;
        }

        // Interface ContradictionConfiguration

        public virtual IProxy MakeContradictionConfigurationProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new ContradictionConfigurationProxy(id, ch, brokers);
        }

        public virtual IStub MakeContradictionConfigurationStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IContradictionConfiguration instance)
        {
            return new ContradictionConfigurationStub(key, id, ch, brokers, instance);
        }

        public virtual IContradictionConfiguration GetContradictionConfigurationInstance(IStub stub)
        {
            // Expects the ContradictionConfigurationStub type created by
            // MakeContradictionConfigurationStub.
            return (stub as ContradictionConfigurationStub).Instance;
        }
    }

    public class InterfaceBrokers : IInterfaceBrokers
    {
        public InterfaceBroker Chconfigi { get; }
        public InterfaceBrokers()
        {
            Chconfigi = new InterfaceBroker();
        }
    }
}
