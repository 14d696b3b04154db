/*
 * Contract that lists building materials as strings, fills a passed-in info by reference, and
 * applies an info.
 */
using System;
using System.Collections.Generic;

namespace MelroBex.Handlers.Attribute
{
    public interface IBuildingMaterialHandler
    {
        IEnumerable<string> ListBuildingMaterials();

        void GetBuildingMaterialInfo(ref BuildingMaterialInfo info);

        void SetBuildingMaterialInfo(BuildingMaterialInfo info);
    }
}
