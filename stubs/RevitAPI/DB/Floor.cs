// A plain stand-in for Revit's API (Autodesk.Revit.DB.Floor): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A floor (slab), read from the model file.</summary>
public class Floor : Element
{
    internal Floor(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
