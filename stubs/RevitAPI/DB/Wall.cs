// A plain stand-in for Revit's API (Autodesk.Revit.DB.Wall): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A wall: a box with a location line along its length.</summary>
public class Wall : Element
{
    internal Wall(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }

    /// <summary>The wall's thickness, in feet.</summary>
    public double Width { get; internal set; }
}
