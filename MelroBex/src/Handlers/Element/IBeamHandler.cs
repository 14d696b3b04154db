/*
 * Read-only contract that lists beams and fills a passed BeamInfo by reference.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface IBeamHandler
    {
        IEnumerable<string> ListBeams();

        void GetBeamInfo(ref BeamInfo info);
    }
}
