/*
 * Exposes one read-only InterfaceBroker property; the marshallers here take this interface and
 * pass it along.
 */
namespace Ixvera.IFace.Chconfigi {
	public interface IInterfaceBrokers {
		InterfaceBroker Chconfigi { get; }
    }
}
