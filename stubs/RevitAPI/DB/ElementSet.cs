// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementSet): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A set of elements (handed to an external command for the elements it should mark on failure).</summary>
public class ElementSet
{
    /// <summary>An empty set.</summary>
    public ElementSet()
    {
    }
}
