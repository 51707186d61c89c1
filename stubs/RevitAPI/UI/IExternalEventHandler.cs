// A plain stand-in for Revit's API (Autodesk.Revit.UI.IExternalEventHandler): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>The work an <see cref="ExternalEvent"/> runs in Revit's API context once it is raised.</summary>
public interface IExternalEventHandler
{
    /// <summary>Runs the work, on Revit's thread, when Revit is next idle after a raise.</summary>
    void Execute(UIApplication app);

    /// <summary>A name for the handler, for Revit's log.</summary>
    string GetName();
}
