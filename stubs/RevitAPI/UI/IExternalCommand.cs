// A plain stand-in for Revit's API (Autodesk.Revit.UI.IExternalCommand): only the members the add-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI;

/// <summary>A command that a ribbon button runs (the button names the class).</summary>
public interface IExternalCommand
{
    /// <summary>
    /// Runs the command. On failure or cancellation <paramref name="message"/> may say why, and
    /// <paramref name="elements"/> may hold the elements to highlight.
    /// </summary>
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}
