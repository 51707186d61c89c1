// A plain stand-in for Revit's API (Autodesk.Revit.Attributes.RegenerationOption): only the members the add-in calls.
namespace Autodesk.Revit.Attributes;

/// <summary>When the model is regenerated during an external command.</summary>
public enum RegenerationOption
{
    /// <summary>Only when the command asks (or a transaction commits).</summary>
    Manual = 1,
}
