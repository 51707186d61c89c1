// A plain stand-in for Revit's API (Autodesk.Revit.DB.TransactionStatus): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>Where a transaction stands.</summary>
public enum TransactionStatus
{
    Uninitialized = 0,
    Started = 1,
    RolledBack = 2,
    Committed = 3,
}
