// A plain stand-in for Revit's API (Autodesk.Revit.UI.TaskDialogCommandLinkId): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>Which command link of a <see cref="TaskDialog"/>.</summary>
public enum TaskDialogCommandLinkId
{
    /// <summary>The first link; choosing it answers <see cref="TaskDialogResult.CommandLink1"/>.</summary>
    CommandLink1 = 1001,

    /// <summary>The second link; choosing it answers <see cref="TaskDialogResult.CommandLink2"/>.</summary>
    CommandLink2 = 1002,
}
