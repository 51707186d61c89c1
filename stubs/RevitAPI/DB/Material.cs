// A plain stand-in for Revit's API (Autodesk.Revit.DB.Material): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A material.</summary>
public class Material : Element
{
    internal Material(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
