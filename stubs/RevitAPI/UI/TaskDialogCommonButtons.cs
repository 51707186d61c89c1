// A plain stand-in for Revit's API (Autodesk.Revit.UI.TaskDialogCommonButtons): only the members the add-in calls.
using System;

namespace Autodesk.Revit.UI;

/// <summary>The standard buttons a <see cref="TaskDialog"/> shows; combine them with |.</summary>
[Flags]
public enum TaskDialogCommonButtons
{
    /// <summary>No standard button.</summary>
    None = 0,

    /// <summary>Yes.</summary>
    Yes = 2,

    /// <summary>No.</summary>
    No = 4,

    /// <summary>Cancel.</summary>
    Cancel = 8,

    /// <summary>Close.</summary>
    Close = 32,
}
