// Stand-in for the maker's Ixvera.Proglibs.Dus, which no registry serves: only the members that
// the library calls.
using System;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        public static void Fatal(string message)
        {
            throw new InvalidOperationException(message);
        }
    }
}
