// A plain stand-in for Revit's API (Autodesk.Revit.DB.Electrical.Conduit): only the members the add-in calls.
namespace Autodesk.Revit.DB.Electrical;

/// <summary>A conduit.</summary>
public class Conduit : MEPCurve
{
    internal Conduit(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
