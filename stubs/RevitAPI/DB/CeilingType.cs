// A plain stand-in for Revit's API (Autodesk.Revit.DB.CeilingType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of a ceiling.</summary>
public class CeilingType : HostObjAttributes
{
    internal CeilingType(Document document, ElementId id, string uniqueId, string name, string familyName, CompoundStructure? structure)
        : base(document, id, uniqueId, name, familyName, structure)
    {
    }
}
