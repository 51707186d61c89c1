// A plain stand-in for Revit's API (Autodesk.Revit.DB.Ceiling): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A ceiling, read from the model file.</summary>
public class Ceiling : Element
{
    internal Ceiling(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
