/*
 * Contract to list sandwiches as strings, fill an info by reference, and apply one.
 */
using System;
using System.Collections.Generic;

namespace MelroBex.Handlers.Attribute
{
    public interface ISandwichHandler
    {
        IEnumerable<string> ListSandwiches();

        void GetSandwichInfo(ref SandwichInfo info);

        void SetSandwichInfo(SandwichInfo info);
    }
}
