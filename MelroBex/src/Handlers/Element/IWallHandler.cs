/*
 * Read-only contract that lists walls and fills a passed WallInfo by reference.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface IWallHandler
    {
        IEnumerable<string> ListWalls();

        void GetWallInfo(ref WallInfo info);
    }
}
