// A plain stand-in for Revit's API (Autodesk.Revit.DB.Plumbing.FlexPipe): only the members the add-in calls.
namespace Autodesk.Revit.DB.Plumbing;

/// <summary>A flexible pipe.</summary>
public class FlexPipe : MEPCurve
{
    internal FlexPipe(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
