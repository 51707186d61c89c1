// A plain stand-in for Revit's API (Autodesk.Revit.UI.TaskDialogResult): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>How the user left a <see cref="TaskDialog"/>.</summary>
public enum TaskDialogResult
{
    /// <summary>Cancel, or the dialog was dismissed without a Close button.</summary>
    Cancel = 2,

    /// <summary>Yes.</summary>
    Yes = 6,

    /// <summary>No.</summary>
    No = 7,

    /// <summary>Close, or the dialog was dismissed while it showed a Close button.</summary>
    Close = 8,

    /// <summary>The first command link.</summary>
    CommandLink1 = 1001,

    /// <summary>The second command link.</summary>
    CommandLink2 = 1002,
}
