// A plain stand-in for Revit's API (Autodesk.Revit.DB.Phase): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A phase of the project.</summary>
public class Phase : Element
{
    internal Phase(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
