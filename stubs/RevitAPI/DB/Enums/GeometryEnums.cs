// Stand-in for Revit's geometry-related enums (ShellLayerType, HorizontalAlign, ViewDetailLevel).
namespace Autodesk.Revit.DB
{
    public enum ShellLayerType
    {
        Interior = 0,
        Exterior = 1,
    }

    public enum HorizontalAlign
    {
        Left = 1,
        Center = 2,
        Right = 4,
    }

    public enum ViewDetailLevel
    {
        Undefined = 0,
        Coarse = 1,
    }
}
