/*
 * Contract to list objects as strings, fill an info by reference, and apply one.
 */
using System;
using System.Collections.Generic;

namespace MelroBex.Handlers.Attribute
{
    public interface IObjectHandler
    {
        IEnumerable<string> ListObjects();

        void GetObjectInfo(ref ObjectInfo info);

        void SetObjectInfo(ObjectInfo info);
    }
}
