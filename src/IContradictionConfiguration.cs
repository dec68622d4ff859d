/*
 * Declares an entry point whose only member hands out an IBuilder.
 */
namespace Ixvera.IFace.Chconfigi {
    public interface IContradictionConfiguration {
        IBuilder OpenBuilder();
    }
}
