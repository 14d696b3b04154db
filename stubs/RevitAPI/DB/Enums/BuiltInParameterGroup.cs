// Stand-in for Revit's BuiltInParameterGroup enum (the groups a parameter is shown under).
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_DATA = -5000100,
        // used by the add-in (TalriTor):
        PG_ADSK_MODEL_PROPERTIES = -5000131,
        PG_GREEN_BUILDING = -5000136,
        PG_STRUCTURAL_ANALYSIS = -5000115,
    }
}
