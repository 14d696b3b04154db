/*
 * Read-only contract that lists shells and fills a passed ShellInfo by reference.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface IShellHandler
    {
        IEnumerable<string> ListShells();

        void GetShellInfo(ref ShellInfo info);
    }
}
