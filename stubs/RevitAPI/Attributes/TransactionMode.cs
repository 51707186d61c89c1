// A plain stand-in for Revit's API (Autodesk.Revit.Attributes.TransactionMode): only the members the add-in calls.
namespace Autodesk.Revit.Attributes;

/// <summary>How an external command's transactions are run.</summary>
public enum TransactionMode
{
    /// <summary>The command starts and ends its own transactions.</summary>
    Manual = 1,
}
