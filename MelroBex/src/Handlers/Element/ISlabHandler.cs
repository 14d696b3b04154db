/*
 * Read-only contract that lists slabs and fills a passed SlabInfo by reference.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface ISlabHandler
    {
        IEnumerable<string> ListSlabs();

        void GetSlabInfo(ref SlabInfo info);
    }
}
