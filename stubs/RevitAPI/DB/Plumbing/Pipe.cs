// A plain stand-in for Revit's API (Autodesk.Revit.DB.Plumbing.Pipe): only the members the add-in calls.
namespace Autodesk.Revit.DB.Plumbing;

/// <summary>A pipe.</summary>
public class Pipe : MEPCurve
{
    internal Pipe(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
