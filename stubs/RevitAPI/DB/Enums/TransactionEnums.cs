// Stand-in for Revit's TransactionStatus, DuplicateTypeAction and StructuralType enums.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3,
        Pending = 4,
        Error = 5,
    }

    public enum DuplicateTypeAction
    {
        Abort = 0,
        UseDestinationTypes = 1,
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Column = 3,
    }
}
