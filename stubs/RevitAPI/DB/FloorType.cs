// A plain stand-in for Revit's API (Autodesk.Revit.DB.FloorType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of a floor.</summary>
public class FloorType : HostObjAttributes
{
    internal FloorType(Document document, ElementId id, string uniqueId, string name, string familyName, CompoundStructure? structure)
        : base(document, id, uniqueId, name, familyName, structure)
    {
    }
}
