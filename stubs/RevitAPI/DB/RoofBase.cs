// A plain stand-in for Revit's API (Autodesk.Revit.DB.RoofBase): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A roof, read from the model file.</summary>
public class RoofBase : Element
{
    internal RoofBase(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
