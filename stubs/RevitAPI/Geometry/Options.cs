// A plain stand-in for Revit's API (Autodesk.Revit.DB.Options): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>What to read when asking an element for its geometry.</summary>
public class Options
{
    /// <summary>Whether geometry objects carry references to the element.</summary>
    public bool ComputeReferences { get; set; }

    /// <summary>The level of detail to draw at.</summary>
    public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;

    /// <summary>Whether objects that are not drawn are included.</summary>
    public bool IncludeNonVisibleObjects { get; set; }
}
