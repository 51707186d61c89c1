// A plain stand-in for Revit's API (Autodesk.Revit.DB.Level): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A level of the building.</summary>
public class Level : Element
{
    internal Level(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }

    /// <summary>The level's height, in feet.</summary>
    internal double Elevation { get; set; }
}
