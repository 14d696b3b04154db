/*
 * Read-only contract that lists roofs and fills a passed RoofInfo by reference.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface IRoofHandler
    {
        IEnumerable<string> ListRoofs();

        void GetRoofInfo(ref RoofInfo info);
    }
}
