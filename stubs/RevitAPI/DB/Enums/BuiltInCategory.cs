// Stand-in for Revit's BuiltInCategory enum (values are Revit's category ids, compared as ints).
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_GenericModel = -2000151,
        OST_Materials = -2000700,
        OST_Schedules = -2000573,
        OST_Views = -2000279,
        OST_Levels = -2000240,
        OST_Lines = -2000051,
        // used by the add-in (TalriTor):
        OST_MultiCategoryTags = -2005020,
        OST_DetailComponents = -2002000,
        OST_DwgLinks = -2009027,
        OST_Dimensions = -2000260,
        OST_SectionBox = -2000301,
        OST_Topography = -2001340,
        OST_ProjectInformation = -2003101,
        OST_SiteLocation = -2001330,
        OST_SWallRectOpening = -2000999,
    }
}
