// A plain stand-in for Revit's API (Autodesk.Revit.DB.WallType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of a wall.</summary>
public class WallType : HostObjAttributes
{
    internal WallType(Document document, ElementId id, string uniqueId, string name, string familyName, CompoundStructure? structure)
        : base(document, id, uniqueId, name, familyName, structure)
    {
    }
}
