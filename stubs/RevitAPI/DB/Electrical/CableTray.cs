// A plain stand-in for Revit's API (Autodesk.Revit.DB.Electrical.CableTray): only the members the add-in calls.
namespace Autodesk.Revit.DB.Electrical;

/// <summary>A cable tray.</summary>
public class CableTray : MEPCurve
{
    internal CableTray(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
