// A plain stand-in for Revit's API (Autodesk.Revit.UI.Result): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>How an external command or application ended.</summary>
public enum Result
{
    /// <summary>It failed; Revit undoes what it did.</summary>
    Failed = -1,

    /// <summary>It completed.</summary>
    Succeeded = 0,

    /// <summary>The user cancelled it; Revit undoes what it did.</summary>
    Cancelled = 1,
}
