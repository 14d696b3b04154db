// Stand-in for Revit's ViewType enum (Revit's numbers).
namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        Section = 117,
        Detail = 118,
        Rendering = 125,
        Internal = 214,
    }
}
