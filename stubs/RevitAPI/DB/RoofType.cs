// A plain stand-in for Revit's API (Autodesk.Revit.DB.RoofType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of a roof.</summary>
public class RoofType : HostObjAttributes
{
    internal RoofType(Document document, ElementId id, string uniqueId, string name, string familyName, CompoundStructure? structure)
        : base(document, id, uniqueId, name, familyName, structure)
    {
    }
}
