// A plain stand-in for Revit's API (Autodesk.Revit.DB.Family): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A loadable family, which its symbols (types) belong to.</summary>
public class Family : Element
{
    internal Family(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
