// A plain stand-in for Revit's API (Autodesk.Revit.UI.IExternalApplication): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>An add-in that Revit starts with itself (named in an .addin manifest) and shuts down with itself.</summary>
public interface IExternalApplication
{
    /// <summary>Called once while Revit starts, before any document is open.</summary>
    Result OnStartup(UIControlledApplication application);

    /// <summary>Called once while Revit shuts down.</summary>
    Result OnShutdown(UIControlledApplication application);
}
